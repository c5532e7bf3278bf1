<page>
<pos name='name'>100,100,500,50</pos>
<pos name='visit'>650,100,150,50</pos>
<pos name='notes'>100,220,700,200</pos>
<pos name='s1'>100,500,40,40</pos>
<pos name='s2'>300,500,40,40</pos>
<pos name='s3'>500,500,40,40</pos>
<pos name='agree'>100,620,40,40</pos>
<pos name='sign_img'>100,800,400,120</pos>
<pos name='sign_date'>550,850,250,50</pos>
</page>
